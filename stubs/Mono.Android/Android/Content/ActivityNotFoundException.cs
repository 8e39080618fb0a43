// Stand-in for the Android host (Mono.Android): Android.Content.ActivityNotFoundException, thrown by StartActivity
// when no app takes the intent. (On Android it derives from AndroidRuntimeException; the stand-in has no such class.)
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/ActivityNotFoundException", DoNotGenerateAcw = true)]
    public partial class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }
}
