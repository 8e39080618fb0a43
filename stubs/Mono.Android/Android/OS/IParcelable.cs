// Stand-in for the Android host (Mono.Android): Android.OS.IParcelable, an object that can travel in an Intent or Bundle.
using Android.Runtime;

namespace Android.OS
{
    public partial interface IParcelable : IJavaObject
    {
    }
}
