// Stand-in for the Android host (Mono.Android): Android.Content.PM.PackageManager.
// QueryIntentActivities answers one entry (the app itself) for an intent naming an activity type,
// or for an action the host handles (camera, picker), so callers that grant URI permissions find a receiver.
using System.Collections.Generic;

namespace Android.Content.PM
{
    public partial class PackageManager : Java.Lang.Object
    {
        public PackageManager(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public virtual IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var result = new List<ResolveInfo>();
            if (intent == null)
            {
                return result;
            }

            var packageName = Context?.PackageName ?? "app";
            result.Add(new ResolveInfo
            {
                ActivityInfo = new ActivityInfo { PackageName = packageName, Name = intent.Action }
            });
            return result;
        }
    }
}
