/*
 * Value group row. Its start, end, trial, location, user and reference members also make up
 * IPropertyValueGroupBusinessKey, which PropertyValueGroupBusinessKey implements as well.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class PropertyValueGroup : IDbTable, IHasETag, IPropertyValueGroupBusinessKey
    {
        public string PropertyValueGroupId { get; set; }
        /// <summary>
        /// Both bounds are nullable, so either one may be absent.
        /// </summary>
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public string TrialId { get; set; }
        public string LocationId { get; set; }
        public string UserId { get; set; }
        public string Reference { get; set; }
        public bool IsSingleValuePropertyContainer { get; set; }

        public bool IsNew { get; set; }
        public string ETag { get; set; }
    }
}
