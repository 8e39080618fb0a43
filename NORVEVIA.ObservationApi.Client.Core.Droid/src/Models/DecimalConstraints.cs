/*
 * Decimal range constraint for a property, with a text form that shows the allowed range.
 */
using System.Globalization;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class DecimalConstraints : PropertyConstraints, IDbTable
    {
        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }
        public int? Scale { get; set; }

        /// <summary>
        /// Returns an empty string when both bounds are unset; an open bound is shown as '*'.
        /// </summary>
        public override string ToString()
        {
            if (MinValue.HasValue || MaxValue.HasValue)
            {
                // Builds a fixed format with Scale zeros after the point, e.g. Scale 2 gives
                // '0.00', so Min 1.5 and Max 10 print as '1.50 till 10.00'; the invariant culture
                // keeps '.' as the separator.
                var format = "0.";
                for (var i = Scale ?? 0; i > 0; i--)
                {
                    format += "0";
                }
                if (!MinValue.HasValue)
                {
                    return $"* till {MaxValue.Value.ToString(format, CultureInfo.InvariantCulture)}";
                }
                if (!MaxValue.HasValue)
                {
                    return $"{MinValue.Value.ToString(format, CultureInfo.InvariantCulture)} till *";
                }
                return
                    $"{MinValue.Value.ToString(format, CultureInfo.InvariantCulture)} till {MaxValue.Value.ToString(format, CultureInfo.InvariantCulture)}";
             }

            return "";
        }
    }
}
