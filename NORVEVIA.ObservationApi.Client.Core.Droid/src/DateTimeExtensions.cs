/*
 * Decides whether a date lies before today, compared by calendar day against today's UTC date.
 */
using System;


namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class DateTimeExtensions
    {
        public static bool IsExpired(this DateTime? dateTime)
        {
            // A null date never counts as expired.
            return dateTime.HasValue && IsExpired(dateTime.Value);
        }

        public static bool IsExpired(this DateTime dateTime)
        {
            return dateTime.Date < DateTime.UtcNow.Date;
        }
    }
}
