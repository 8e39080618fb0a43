// Stand-in for the Android host (Mono.Android): Android.Content.PM.PackageInfoFlags of PackageManager queries.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        None = 0,
        Activities = 1,
        MetaData = 128,
        MatchDefaultOnly = 65536
    }
}
