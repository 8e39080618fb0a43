// Stand-in for the Android host (Mono.Android): Android.OS.IBinder, the interface a bound service hands out.
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/IBinder")]
    public partial interface IBinder : IJavaObject
    {
    }
}
