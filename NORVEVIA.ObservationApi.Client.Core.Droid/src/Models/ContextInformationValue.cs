/*
 * Holds one context value for an item and a header in one of three typed columns, and renders it
 * as text.
 */
using System;
using System.Globalization;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ContextInformationValue : IDbTable
    {
        public string Id { get; set; }
        public string ContextInformationItemId { get; set; }
        public string HeaderId { get; set; }
        public string StringValue { get; set; }
        public decimal? DecimalValue { get; set; }
        public DateTime? DateValue { get; set; }

        /// <summary>
        /// Checks StringValue, then DecimalValue, then DateValue and returns the first one that is
        /// set, so a non-null StringValue wins even when it is empty; with none set the result is
        /// an empty string.
        /// </summary>
        public string GetDisplayValue()
        {
            if (StringValue != null)
            {
                return StringValue;
            }
            if (DecimalValue.HasValue)
            {
                return Convert.ToString(DecimalValue, CultureInfo.CurrentCulture);
            }
            if (DateValue.HasValue)
            {
                return DateValue?.ToLocaleFormattedDateString(true) ?? string.Empty;
            }
            return string.Empty;
        }
    }
}
