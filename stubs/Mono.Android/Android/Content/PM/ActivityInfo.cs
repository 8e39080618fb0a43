// Stand-in for the Android host (Mono.Android): Android.Content.PM.ActivityInfo, what the manifest says of an activity.
namespace Android.Content.PM
{
    public partial class ActivityInfo : Java.Lang.Object
    {
        public ActivityInfo()
        {
        }

        public string Name { get; set; }

        public string PackageName { get; set; }
    }
}
