// Stand-in for the Android host (Mono.Android): IJavaObject, a managed object with a Java peer.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }
}
