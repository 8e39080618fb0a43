// Stand-in for the Android host (Mono.Android): Android.Content.PM.ResolveInfo, one activity that can handle an intent.
namespace Android.Content.PM
{
    public partial class ResolveInfo : Java.Lang.Object
    {
        public ResolveInfo()
        {
        }

        public ActivityInfo ActivityInfo { get; set; }
    }
}
