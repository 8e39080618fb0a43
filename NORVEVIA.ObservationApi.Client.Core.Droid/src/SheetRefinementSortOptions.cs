/*
 * Holds the sort settings of a refinement: a sort order, an optional sort property id and a
 * subitem sort order, all three used by equality and hashing. The item variant stores its subitem
 * order. The subitem variant always reports Default and discards other values, since subitems
 * cannot have subitems. CopyFrom takes the values from another instance of either kind.
 */
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public abstract class SheetRefinementSortOptions
    {
        public abstract SubitemSortOrder SubitemSortOrder { get; set; }
        public abstract void CopyFrom(SheetRefinementSortOptions original);

        public SortOrder SortOrder { get; set; }
        public string SortPropertyId { get; set; }


        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact runtime types must match, so item and subitem options never compare equal even
            // with identical values.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((SheetRefinementSortOptions) obj);
        }

        protected bool Equals(SheetRefinementSortOptions other)
        {
            return SortOrder == other.SortOrder && SubitemSortOrder == other.SubitemSortOrder && string.Equals(SortPropertyId, other.SortPropertyId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same three fields Equals compares; unchecked lets the
                // multiplications by 397 wrap on overflow instead of throwing.
                var hashCode = (int) SortOrder;
                hashCode = (hashCode * 397) ^ (int) SubitemSortOrder;
                hashCode = (hashCode * 397) ^ (SortPropertyId != null ? SortPropertyId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

    public class SheetRefinementItemSortOptions : SheetRefinementSortOptions
    {

        private SubitemSortOrder _subItemSortOrder;

        public override SubitemSortOrder SubitemSortOrder
        {
            get => _subItemSortOrder;
            set => _subItemSortOrder = value;
        }

        public override void CopyFrom(SheetRefinementSortOptions original)
        {
            _subItemSortOrder = original.SubitemSortOrder;
            // The id is copied into a new string; null stays null.
            SortPropertyId = original.SortPropertyId == null ? null : new string(original.SortPropertyId.ToCharArray());
            SortOrder = original.SortOrder;
        }
    }

    public class SheetRefinementSubitemSortOptions : SheetRefinementSortOptions
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public override SubitemSortOrder SubitemSortOrder
        {
            // Always Default; setting a non-default value only logs it and discards it.
            get => SubitemSortOrder.Default;
            set
            {
                if(value != SubitemSortOrder.Default)
                    Log.Info(m => m("It is not allowed to set {0} to {1} for {2} - subitems cannot have subitems", nameof(SubitemSortOrder), value, nameof(SheetRefinementSubitemSortOptions)));
            }
        }

        public override void CopyFrom(SheetRefinementSortOptions original)
        {
            // SubitemSortOrder is not copied, since this variant fixes it at Default.
            SortPropertyId = original.SortPropertyId == null ? null : new string(original.SortPropertyId.ToCharArray());
            SortOrder = original.SortOrder;
        }
    }
}
