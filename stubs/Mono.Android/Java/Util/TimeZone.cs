// Stand-in for the Android host (Mono.Android): Java.Util.TimeZone, a zone with a fixed offset from UTC.
using System;
using Android.Runtime;

namespace Java.Util
{
    [Register("java/util/TimeZone", DoNotGenerateAcw = true)]
    public abstract partial class TimeZone : Java.Lang.Object
    {
        /// <summary>
        /// The machine's zone, with its standard offset.
        /// </summary>
        public static TimeZone Default =>
                new SimpleTimeZone((int)TimeZoneInfo.Local.BaseUtcOffset.TotalMilliseconds, TimeZoneInfo.Local.Id);

        public abstract int RawOffset { get; set; }

        public string ID { get; set; }
    }
}
