/*
 * Item row, which may be a subitem of another item through ParentItemId.
 */
using Newtonsoft.Json;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class Item : IDbTable, IHasETag
    {
        public string ItemId { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Barcode { get; set; }
        public string ParentItemId { get; set; }
        public bool IsNew { get; set; }
        public string ETag { get; set; }

        /// <summary>
        /// Not a column: HasSubitems starts false and must be set by the caller. The two flags
        /// below derive from ParentItemId, so exactly one of them is true.
        /// </summary>
        [Ignore] public bool HasSubitems { get; set; } = false;
        [Ignore] public bool IsParentItem => ParentItemId == null;
        [Ignore] public bool IsSubitem => ParentItemId != null;

        public override string ToString()
        {
            return $"Item: '{ItemId}'";
        }
    }
}
