// Stand-in for the Android host (AndroidX): AndroidX.Lifecycle.ILifecycleOwner (the namespace is imported by the UI
// library; nothing of it is called).
using Android.Runtime;

namespace AndroidX.Lifecycle
{
    public partial interface ILifecycleOwner : IJavaObject
    {
    }
}
