// Stand-in for the Android host (Mono.Android): Extensions.JavaCast. On a device it asks the Java
// peer for a wrapper of another type; here every view is its own managed object, so it is a cast.
namespace Android.Runtime
{
    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }
}
