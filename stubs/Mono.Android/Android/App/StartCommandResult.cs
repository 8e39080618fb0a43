// Stand-in for the Android host (Mono.Android): Android.App.StartCommandResult, what to do after a killed service.
namespace Android.App
{
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }
}
