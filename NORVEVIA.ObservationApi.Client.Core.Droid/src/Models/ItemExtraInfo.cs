/*
 * Extra key-value info for an item; the values live in an ignored array beside a stored JSON
 * string column.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ItemExtraInfo : IDbTable, IHasETag
    {
        private ItemExtraInfoValue[] _values;
        public string ItemId { get; set; }
        public string ExtraInfoValuesJsonData { get; set; }
        [Ignore]
        public ItemExtraInfoValue[] Values
        {
            // Never returns null: an unset array reads as a new empty array on each call, so
            // callers can enumerate it without checks.
            get => _values ?? new ItemExtraInfoValue[0];
            set => _values = value;
        }
        public string ETag { get; set; }
    }

    public class ItemExtraInfoValue
    {
        public int Sequence { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class ItemExtraInfoDisplayData
    {
        public string DisplayName { get; set; }
        public ItemExtraInfoValue[] ExtraInfoValues { get; set; }
    }
}
