/*
 * Holds only the six members of IPropertyValueGroupBusinessKey, without the id, ETag or flags that
 * PropertyValueGroup adds.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class PropertyValueGroupBusinessKey : IPropertyValueGroupBusinessKey
    {
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public string TrialId { get; set; }
        public string LocationId { get; set; }
        public string UserId { get; set; }
        public string Reference { get; set; }
    }
}
