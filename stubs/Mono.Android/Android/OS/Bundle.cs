// Stand-in for the Android host (Mono.Android): Android.OS.Bundle, saved state and arguments.
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/Bundle", DoNotGenerateAcw = true)]
    public sealed partial class Bundle : Java.Lang.Object
    {
        public Bundle()
        {
        }
    }
}
