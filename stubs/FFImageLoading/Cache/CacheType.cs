// Stand-in for the Xamarin.FFImageLoading package: FFImageLoading.Cache.CacheType, which caches an image operation
// uses (the UI library imports the namespace).
namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}
