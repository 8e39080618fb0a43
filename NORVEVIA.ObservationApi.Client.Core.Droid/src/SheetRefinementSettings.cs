/*
 * Captures one set of sheet refinement choices: item refinement, item and subitem sort, filter,
 * and the three lists of visible property ids. CopyFrom takes a snapshot from another instance,
 * and Equals compares two snapshots by value, so a caller can tell whether anything changed.
 */
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary> This class holds any temporary changes that might have been set when opening Refine </summary>
    public class SheetRefinementSettings
    {
        /// <summary>
        /// Builds fresh sort and filter option objects and fills them through their CopyFrom, so
        /// later edits to this instance's option objects do not reach the source's objects. The
        /// three visible-id arrays are assigned by reference, so both instances share the same
        /// arrays.
        /// </summary>
        public void CopyFrom(SheetRefinementSettings source)
        {
            ItemRefinement = source.ItemRefinement;

            var newItemSortOptions = new SheetRefinementItemSortOptions();
            newItemSortOptions.CopyFrom(source.ItemSortOptions);
            ItemSortOptions = newItemSortOptions;

            var newSubItemSortOptions = new SheetRefinementSubitemSortOptions();
            newSubItemSortOptions.CopyFrom(source.SubitemSortOptions);

            // A null source filter leaves a new filter with operator None rather than null, so
            // FilterOptions is non-null after any CopyFrom.
            var newFilterOptions = new RefinementFilterOptions() { FilterOperator = RefineFilterOperator.None };
            if (source.FilterOptions != null)
            {
                newFilterOptions.CopyFrom(source.FilterOptions);
            }
            FilterOptions = newFilterOptions;

            SubitemSortOptions = newSubItemSortOptions;
            VisibleItemPropertyIds = source.VisibleItemPropertyIds;
            VisibleSubitemPropertyIds = source.VisibleSubitemPropertyIds;
            VisibleOverviewPropertyIds = source.VisibleOverviewPropertyIds;
        }

        public ItemRefinement ItemRefinement { get; set; }

        public SheetRefinementItemSortOptions ItemSortOptions { get; set; }

        public SheetRefinementSubitemSortOptions SubitemSortOptions { get; set; }

        public RefinementFilterOptions FilterOptions { get; set; }

        public string[] VisibleItemPropertyIds { get; set; }

        public string[] VisibleSubitemPropertyIds { get; set; }

        public string[] VisibleOverviewPropertyIds { get; set; }

        /// <summary>
        /// Compares the sort options field by field: order, subitem order and property id. A null
        /// filter is treated as operator None with a null property id. The visible-id arrays are
        /// compared element by element in order. The sort option objects and all three arrays must
        /// be non-null on both sides, because SequenceEqual throws on a null source or other
        /// sequence.
        /// </summary>
        protected bool Equals(SheetRefinementSettings other)
        {
            return
                ItemRefinement == other.ItemRefinement &&
                ItemSortOptions.SortOrder == other.ItemSortOptions.SortOrder &&
                ItemSortOptions.SubitemSortOrder == other.ItemSortOptions.SubitemSortOrder &&
                string.Equals(ItemSortOptions.SortPropertyId, other.ItemSortOptions.SortPropertyId) &&
                SubitemSortOptions.SortOrder == other.SubitemSortOptions.SortOrder &&
                SubitemSortOptions.SubitemSortOrder == other.SubitemSortOptions.SubitemSortOrder &&
                string.Equals(SubitemSortOptions.SortPropertyId, other.SubitemSortOptions.SortPropertyId) &&
                (FilterOptions?.FilterOperator ?? RefineFilterOperator.None) == (other.FilterOptions?.FilterOperator ?? RefineFilterOperator.None) &&
                string.Equals(FilterOptions?.FilterPropertyId, other.FilterOptions?.FilterPropertyId) &&
                VisibleItemPropertyIds.SequenceEqual(other.VisibleItemPropertyIds) &&
                VisibleSubitemPropertyIds.SequenceEqual(other.VisibleSubitemPropertyIds) &&
                VisibleOverviewPropertyIds.SequenceEqual(other.VisibleOverviewPropertyIds);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((SheetRefinementSettings)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-by-397 steps wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = (int)ItemRefinement;
                hashCode = (hashCode * 397) ^ (ItemSortOptions != null ? ItemSortOptions.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SubitemSortOptions != null ? SubitemSortOptions.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (VisibleItemPropertyIds != null ? VisibleItemPropertyIds.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (VisibleSubitemPropertyIds != null ? VisibleSubitemPropertyIds.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (VisibleOverviewPropertyIds != null ? VisibleOverviewPropertyIds.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
