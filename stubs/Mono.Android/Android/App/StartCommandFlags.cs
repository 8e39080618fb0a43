// Stand-in for the Android host (Mono.Android): Android.App.StartCommandFlags, how a service start command came.
using System;

namespace Android.App
{
    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }
}
