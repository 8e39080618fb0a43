// Stand-in for the Android host (Mono.Android): Android.Content.FileCreationMode (Context.GetSharedPreferences etc.).
using System;

namespace Android.Content
{
    [Flags]
    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
        MultiProcess = 4
    }
}
