/*
 * Wraps a decimal, string or date-time value so that property values can be sorted through
 * IComparable. Values compare only with others of the same type: decimals numerically, strings
 * case-insensitively under the invariant culture, and dates chronologically. Values of differing
 * types compare as equal, and any argument that is not a SortValue, including null, makes this
 * value sort after it.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core
{
    [Serializable]
    public class SortValue : IComparable
    {
        public enum SortType
        {
            Decimal,
            String,
            DateTime
        }

        private decimal _decimalValue;
        private string _stringValue;
        private SortType _sortType;
        private DateTime _dateTimeValue;
        public decimal DecimalValue => _decimalValue;
        public string StringValue => _stringValue;
        public SortType Type => _sortType;
        public DateTime DateTimeValue => _dateTimeValue;

        public SortValue(string stringValue)
        {
            _stringValue = stringValue;
            _decimalValue = 0;
            _sortType = SortType.String;
        }

        /// <summary>
        /// Integer arguments such as 1 or 0 bind here through implicit conversion, so booleans and
        /// photo flags sort as decimals.
        /// </summary>
        public SortValue(decimal decimalValue)
        {
            _decimalValue = decimalValue;
            _sortType = SortType.Decimal;
        }

        public SortValue(DateTime dateTimeValue)
        {
            _dateTimeValue = dateTimeValue;
            _sortType = SortType.DateTime;
        }

        public int CompareTo(object obj)
        {
            if (!(obj is SortValue otherSortValue))
                return 1;

            if (otherSortValue.Type == this.Type)
            {
                if (this.Type == SortType.Decimal)
                {
                    return this.DecimalValue.CompareTo(otherSortValue.DecimalValue);
                }
                if (this.Type == SortType.String)
                {
                    return string.Compare(this.StringValue, otherSortValue.StringValue, StringComparison.InvariantCultureIgnoreCase);
                }
                if (this.Type == SortType.DateTime)
                {
                    return DateTime.Compare(this.DateTimeValue, otherSortValue.DateTimeValue);
                }
                return 0;
            }
            else
            {
                // Mixed types return 0, so a decimal 5 and a string "a" are treated as equal and
                // their relative order is left to the sort.
                return 0;
            }
        }
    }
}
