// Stand-in for the Android host (Mono.Android): Android.Content.IDialogInterface, what a dialog offers its listeners.
using Android.Runtime;

namespace Android.Content
{
    public partial interface IDialogInterface : IJavaObject
    {
        void Cancel();
        void Dismiss();
    }
}
