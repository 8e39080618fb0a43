// Stand-in for the Android host (Mono.Android): Android.App.ProgressDialogStyle.
namespace Android.App
{
    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }
}
