// Stand-in for the Android host (Mono.Android): AndroidX.Core.Content.ContextCompat, context helpers for every API level.
using Android.Content;
using Android.Runtime;

namespace AndroidX.Core.Content
{
    [Register("androidx/core/content/ContextCompat", DoNotGenerateAcw = true)]
    public partial class ContextCompat : Java.Lang.Object
    {
        public static int CheckSelfPermission(Context context, string permission)
        {
            return (int)context.CheckSelfPermission(permission);
        }
    }
}
