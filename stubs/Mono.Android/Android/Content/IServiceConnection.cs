// Stand-in for the Android host (Mono.Android): Android.Content.IServiceConnection, told when a bound service connects.
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/ServiceConnection")]
    public partial interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }
}
