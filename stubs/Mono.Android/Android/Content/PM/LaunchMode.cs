// Stand-in for the Android host (Mono.Android): Android.Content.PM.LaunchMode of an activity.
namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }
}
