// Stand-in for the Android host (Mono.Android): Java.Util.SimpleTimeZone, a zone with a fixed offset (no daylight saving).
using Android.Runtime;

namespace Java.Util
{
    [Register("java/util/SimpleTimeZone", DoNotGenerateAcw = true)]
    public partial class SimpleTimeZone : TimeZone
    {
        /// <summary>
        /// rawOffset is in milliseconds, as in Java.
        /// </summary>
        public SimpleTimeZone(int rawOffset, string id)
        {
            RawOffset = rawOffset;
            ID = id;
        }

        public override int RawOffset { get; set; }
    }
}
