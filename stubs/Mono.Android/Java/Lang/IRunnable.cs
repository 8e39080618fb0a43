// Stand-in for the Android host (Mono.Android): Java.Lang.IRunnable, a unit of work to run.
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/Runnable")]
    public partial interface IRunnable : IJavaObject
    {
        void Run();
    }
}
