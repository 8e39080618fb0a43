/*
 * Turns the gap between two UTC instants into a short remaining-time label by counting whole
 * calendar days inclusively. It returns an empty string once the expiration day has passed, and
 * throws ArgumentException if either value is not of UTC kind.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public static class ExpirationDateTimeUtilsEx
    {
        public static string CreateExpiredDisplayString(DateTime now, DateTime expirationDateTime)
        {
            if (now.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("expected UTC kind", nameof(now));
            }

            if (expirationDateTime.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("expected UTC kind", nameof(expirationDateTime));
            }
	
            // Only calendar dates are compared, so an expiration earlier today still counts as not
            // expired.
            if (now.Date > expirationDateTime.Date)
            {
                return "";
            }

            var timeSpan = expirationDateTime.Date - now.Date;
            // Adding one day makes the count inclusive: expiring today gives "1 day", and expiring
            // tomorrow gives "2 days".
            timeSpan = timeSpan.Add(TimeSpan.FromDays(1));

            // Example: an expiration 10 days after today gives 11 days, and Ceiling(11/7) yields
            // "2 weeks". An expiration 9 days after today gives exactly 10 and falls through to
            // "10 days".
            if (timeSpan.TotalDays > 10)
            {
                return $"{(int) Math.Ceiling(timeSpan.TotalDays/7)} weeks";
            }

            if (timeSpan.TotalDays > 0)
            {
                var days = (int) timeSpan.TotalDays;
                if (days > 1)
                {
                    return $"{days} days";
                }
                return "1 day";
            }

            if (timeSpan.TotalHours > 1)
            {
                var hours = (int) timeSpan.TotalHours;
                if (hours > 1)
                {
                    return $"{hours} hours";
                }
                return "1 hour";
            }

            if (timeSpan.TotalHours >= 1)
            {
                return "1 hour";
            }

            if (timeSpan.TotalMinutes > 1)
            {
                var minutes = (int) timeSpan.TotalMinutes;
                if (minutes > 1)
                {
                    return $"{minutes} minutes";
                }
                return "1 minute";
            }

            return "1 minute";
        }
    }
}
