// Stand-in for the Android host (AndroidX): AndroidX.Fragment.App.FragmentTransit, the transition of a transaction.
namespace AndroidX.Fragment.App
{
    public enum FragmentTransit
    {
        Unset = -1,
        None = 0,
        EnterMask = 4096,
        ExitMask = 8192,
        FragmentOpen = 4097,
        FragmentClose = 8194,
        FragmentFade = 4099
    }
}
