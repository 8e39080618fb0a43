// Stand-in for the Android host (Mono.Android): Java.Text.DateFormat, formats a Date in a time zone.
using System;
using System.Globalization;
using Android.Runtime;

namespace Java.Text
{
    [Register("java/text/DateFormat", DoNotGenerateAcw = true)]
    public partial class DateFormat : Java.Lang.Object
    {
        private readonly string _pattern;

        /// <summary>
        /// pattern is a .NET date pattern of the current culture, e.g. its short date "d".
        /// </summary>
        internal DateFormat(string pattern)
        {
            _pattern = pattern;
            TimeZone = Java.Util.TimeZone.Default;
        }

        public Java.Util.TimeZone TimeZone { get; set; }

        /// <summary>
        /// The zone's offset (milliseconds, not always whole minutes) is added to the instant, which
        /// is then shown as a wall-clock time.
        /// </summary>
        public string Format(Java.Util.Date date)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(date.Time + TimeZone.RawOffset).UtcDateTime
                    .ToString(_pattern, CultureInfo.CurrentCulture);
        }
    }
}
