/*
 * Holds a filter operator and a property id and compares instances by value: two instances are
 * equal when both fields match, and the hash combines the same two fields so equal instances hash
 * alike. CopyFrom overwrites both fields from another instance.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class RefinementFilterOptions
    {
        public RefineFilterOperator FilterOperator { get; set; }
        public string FilterPropertyId { get; set; }
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact runtime type, so a subclass instance never equals a base instance
            // even when the fields match.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((RefinementFilterOptions)obj);
        }
        protected bool Equals(RefinementFilterOptions other)
        {
            return FilterOperator == other.FilterOperator && string.Equals(FilterPropertyId, other.FilterPropertyId);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // For example, operator value 2 with a null id gives 2*397 ^ 0 = 794. Unchecked
                // lets the multiply wrap instead of throwing.
                return ((int)this.FilterOperator * 397) ^ (this.FilterPropertyId != null ? this.FilterPropertyId.GetHashCode() : 0);
            }
        }

        public void CopyFrom(RefinementFilterOptions original)
        {
            // Original must not be null. A null id stays null; otherwise a new string with the
            // same characters is assigned.
            var filterPropertyId = original.FilterPropertyId == null
                ? null
                : new string(original.FilterPropertyId.ToCharArray());
            this.FilterPropertyId = filterPropertyId;
            this.FilterOperator = original.FilterOperator;
        }
    }
}
