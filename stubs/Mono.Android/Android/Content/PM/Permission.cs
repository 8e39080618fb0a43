// Stand-in for the Android host (Mono.Android): Android.Content.PM.Permission, a permission check's result.
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
