/*
 * Formats a date with the device locale's date format through Android's DateFormat; a null
 * nullable date gives an empty string.
 */
using System;
using Android.App;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class OperatingSystemSpecificDateExtensions
    {
        public static string ToLocaleFormattedDateString(this DateTime? date, bool displayAsUtc = true)
        {
            if (!date.HasValue)
            {
                return string.Empty;
            }

            return ToLocaleFormattedDateString(date.Value, displayAsUtc);
        }

        public static string ToLocaleFormattedDateString(this DateTime date, bool displayAsUtc = true)
        {
            // The value is relabelled as UTC, not converted, so a local 10:00 is treated as 10:00
            // UTC.
            date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            var dateTimeOffset = new DateTimeOffset(date);
            var time = dateTimeOffset.ToUnixTimeMilliseconds();
            var dateFormat = Android.Text.Format.DateFormat.GetDateFormat(Application.Context);
            var dateTime = new Java.Util.Date(time);
            // When displayAsUtc is false, the formatter keeps its own time zone.
            dateFormat.TimeZone = displayAsUtc ? new Java.Util.SimpleTimeZone(2, "UTC") : dateFormat.TimeZone;
            return dateFormat.Format(dateTime);
        }
    }
}
