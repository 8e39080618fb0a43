// Stand-in for the Android host (Mono.Android): Java.IO.ISerializable, a Java object that can be serialized.
using Android.Runtime;

namespace Java.IO
{
    public partial interface ISerializable : IJavaObject
    {
    }
}
