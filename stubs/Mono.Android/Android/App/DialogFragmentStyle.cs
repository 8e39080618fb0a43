// Stand-in for the Android host (Mono.Android): Android.App.DialogFragmentStyle, the styles of a dialog fragment.
namespace Android.App
{
    public enum DialogFragmentStyle
    {
        Normal = 0,
        NoTitle = 1,
        NoFrame = 2,
        Input = 3
    }
}
