// Stand-in for the Android host (Mono.Android): Java.Util.Date, milliseconds since 1970-01-01 UTC.
using Android.Runtime;

namespace Java.Util
{
    [Register("java/util/Date", DoNotGenerateAcw = true)]
    public partial class Date : Java.Lang.Object
    {
        public Date(long date)
        {
            Time = date;
        }

        public long Time { get; set; }
    }
}
