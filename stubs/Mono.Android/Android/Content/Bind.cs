// Stand-in for the Android host (Mono.Android): Android.Content.Bind, the flags of Context.BindService.
using System;

namespace Android.Content
{
    [Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1,
        DebugUnbind = 2,
        NotForeground = 4,
        AboveClient = 8,
        AllowOomManagement = 16,
        WaivePriority = 32,
        Important = 64,
        AdjustWithActivity = 128
    }
}
